/*
 * Handles the per-row replacement choices on a wizard page that swaps materials in recipe
 * compositions. The choices covered are the replacement type, the replacement material, the
 * product version, amount edits and row removal, plus the form fields for action and flags. Edits
 * go into the row objects in _sharedState.CompositionRows and set HasPendingChanges on both the
 * view model and the shared state. Picking a material resolves product masters through API calls
 * and cached lookups, then checks the pick against the other rows. If a check fails, the row's
 * earlier replacement data is put back. Flag toggles are also written to user settings as JSON.
 */
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Changing the replacement type drops every replacement value, because the earlier pick
    /// belongs to the old type.
    /// </summary>
    private async Task SelectedReplaceBy(BatchProcessingChangeCompositionMaterialRow row, NorrorelDomainType domainType)
    {
        row.ReplaceByTypeName = domainType.Name;
        row.ReplaceWithMaterialId = null;
        row.ReplaceWithProductId = null;
        row.ReplaceWithVersion = null;
        row.ReplaceWithVersionLinkedProducts = null;

        // The version column is shown only while at least one row replaces by Product.
        ReplaceWithVersionColumnVisible = _sharedState.CompositionRows.Any(x => x.ReplaceByTypeName == BestmixDomainType.Product.Name);
        NotifyOfPropertyChange(() => IsReplaceDeclarationActionEnabled);

        // When declaration replacement stops being allowed, the checkbox, the shared state and the
        // stored user setting are all set to false so the three stay in step.
        if (!IsReplaceDeclarationActionEnabled)
        {
            ReplaceDeclaration = false;
            _sharedState.ReplaceDeclaration = false;
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_BatchProcessingReplaceDeclaration.Name, false.ToJson());
        }
        
    }

    private async Task SetReplaceWithMaterial(BatchProcessingChangeCompositionMaterialRow row, IListObject? material)
    {
        // Snapshot of the row's current replacement values, taken before anything is overwritten,
        // so a failed check can restore the previous pick.
        var oldRowData = new OldReplaceCompositionMaterialData(row);

        IListObject? selectedMaterial = material;
        
        // These values are set before validation; every failing path below either restores them
        // from the snapshot or clears them.
        row.ReplaceWithMaterialId = selectedMaterial?.Id;
        row.ReplaceByMaterialTypeName = selectedMaterial?.GetMappedDomainType().DomainObjectType.Name;
        // Starts as an empty list and is filled only for the Product type.
        row.ReplaceWithVersionLinkedProducts = [];
        
        // For the Product type the pick is a product master, and the master's linked products are
        // fetched (through the cache) to find the version to use.
        if (row.ReplaceByTypeName == BestmixDomainType.Product.Name)
        {
            // A null pick clears the row fully instead of restoring the snapshot.
            if (material is null)
            {
                ClearReplaceWithValue(row);
                return;
            }

            var linkedProducts = await GetLinkedProducts(material);
            if (!ValidateLinkedProducts(linkedProducts))
            {
                ClearReplaceWithValue(row, oldRowData);
                return;
            }
            
            // The active linked product replaces the pick. If none is marked active, material
            // becomes null and the else-if branch below restores the snapshot.
            material = linkedProducts.FirstOrDefault(x => x.ActiveVersion)!;
            row.ReplaceWithVersionLinkedProducts.AddRange(linkedProducts);
        }

        // Reached by every non-null pick and by a null pick for non-Product types, including picks
        // that are rolled back below.
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        if (material is not null)
        {
            // The id is the user's pick, so for Product it is the master's id and not the resolved
            // linked product's id.
            var materialId = selectedMaterial!.Id;
            var materialTypeName = row.ReplaceByTypeName;
            // For ActiveProduct the master id is sent to the API, the first returned id becomes
            // the product id, and the typed id is built as ProductMaster.
            if (materialTypeName == BestmixDomainType.ActiveProduct.Name)
            {
                var activeProductIds = await DetermineActiveProductByProductMaster([materialId]);
                // A null or empty result clears the row without restoring the snapshot.
                if (activeProductIds.IsNullOrEmpty())
                {
                    ClearReplaceWithValue(row: row);
                    return;
                }

                row.ReplaceWithProductId = activeProductIds.First();
                materialTypeName = BestmixDomainType.ProductMaster.Name;
            }

            // Product picks are also keyed by ProductMaster, so the duplicate check compares
            // masters.
            if (materialTypeName == BestmixDomainType.Product.Name)
            {
                materialTypeName = BestmixDomainType.ProductMaster.Name;
            }

            var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
            // Rejects the pick when another row already replaces with the same typed id. Example:
            // two rows both picking product master 12 as Product both yield ProductMaster/12, so
            // the second is refused.
            if (!ValidateMaterialsToReplaceWith(row, materialTypedId))
            {
                ClearReplaceWithValue(row, oldRowData);
                return;
            }
            
            row.ReplaceWithMaterialId = selectedMaterial!.Id;
            row.ReplaceByMaterialTypeName = ((IMapsToDomainType) selectedMaterial).GetMappedDomainType().DomainObjectType.Name;
            // For Product, the product id is the active linked product's id, not the master's.
            if (row.ReplaceByTypeName == BestmixDomainType.Product.Name) row.ReplaceWithProductId = material.Id;
            // The version comes from the product if there is one, otherwise from the material, and
            // stays null if neither implements IHasVersion.
            row.ReplaceWithVersion = ((object)(row.ReplaceWithProduct ?? row.ReplaceWithMaterial) as IHasVersion)?.DisplayVersion;
        }
        else if (selectedMaterial is not null)
        {
            ClearReplaceWithValue(row, oldRowData);
        }
        else
        {
            ClearReplaceWithValue(row);
        }
    }

    /// <summary>
    /// A version cell edit is applied only when the row already has a replacement material and the
    /// new cell value is a ListProduct; any other value is ignored.
    /// </summary>
    private Task OnReplaceWithVersionEdited(RowCellValue value)
    {
        if (value.CurrentRow is BatchProcessingChangeCompositionMaterialRow row &&
            row.ReplaceWithMaterialId is not null &&
            value.CellValue is ListProduct material)
        {
            row.ReplaceWithProductId = material.Id;
            row.ReplaceWithVersion = material.Version;
            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Without a snapshot all five replacement values become null; with one they are copied back.
    /// ReplaceByTypeName is left as it is in both cases.
    /// </summary>
    private static void ClearReplaceWithValue(BatchProcessingChangeCompositionMaterialRow row, OldReplaceCompositionMaterialData? oldRowData = null)
    {
        row.ReplaceWithMaterialId = oldRowData?.ReplaceWithMaterialId;
        row.ReplaceByMaterialTypeName = oldRowData?.ReplaceByMaterialTypeName;
        row.ReplaceWithProductId = oldRowData?.ReplaceWithProductId;
        row.ReplaceWithVersion = oldRowData?.ReplaceWithVersion;
        row.ReplaceWithVersionLinkedProducts = oldRowData?.ReplaceWithVersionLinkedProducts;
    }

    /// <summary>
    /// Results are cached per product master id in a field, so repeated picks of the same master
    /// reuse the first answer and skip the API call.
    /// </summary>
    private async Task<IList<ListProduct>> GetLinkedProducts(IListObject productMaster)
    {
        if (!_linkedProductsByProductMasterIdCache.TryGetValue(productMaster.Id, out var linkedProducts))
        {
            // The list is sorted by Version ascending before caching, which fixes the order of the
            // version choices stored on the row.
            linkedProducts = (await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(productMaster.Id)))
                .Result.Json.FromJson<List<ListProduct>>()
                .OrderBy(x => x.Version)
                .ToList();
            _linkedProductsByProductMasterIdCache[productMaster.Id] = linkedProducts;
        }

        return linkedProducts;
    }

    private bool ValidateLinkedProducts(IList<ListProduct> linkedProducts)
    {
        // An empty or null list shows a warning message and reports failure, so the caller
        // restores the snapshot.
        if (linkedProducts.IsNullOrEmpty())
        {
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_NoProductsForMaster, NorrorelTranslateToken.MsgBox_NoProductsForMasterTitle, MsgBoxButton.Ok, MsgBoxImage.Exclamation);
            return false;
        }

        return true;
    }

    private bool ValidateMaterialsToReplaceWith(BatchProcessingChangeCompositionMaterialRow row, NorrorelTypedId materialTypedId)
    {
        // The selected row's recipe master guid. It is null when the replacement is not a
        // ListRecipe, and then the guid rule below cannot match.
        var recipeMasterGuid = (row.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;
        foreach (var compositionRow in _sharedState.CompositionRows)
        {
            // The row being edited is skipped so it is not compared with itself.
            if (row == compositionRow) continue;

            var compositionRowMasterGuid = (compositionRow.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;
            bool selectedForSameTypedIdReplacement = materialTypedId == compositionRow.ReplaceWithMaterialTypedId;
            // With recipe versions on, two different versions of one recipe share a
            // FormulaMasterGuid and count as the same replacement.
            bool selectedAsRecipeWithSameMasterGuidReplacement =
                _appSettings.UseRecipeVersions &&
                recipeMasterGuid is not null &&
                compositionRowMasterGuid is not null &&
                recipeMasterGuid == compositionRowMasterGuid;

            if (selectedForSameTypedIdReplacement || selectedAsRecipeWithSameMasterGuidReplacement)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplaceWith_Message, NorrorelTranslateToken.NullToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return false;
            }
        }

        return true;
    }

    private async Task<List<int>?> DetermineActiveProductByProductMaster(List<int> productMasterIds)
    {
        // Sends the master ids along with the ProductMaster type name. The deserialized list may
        // be null, which callers test with IsNullOrEmpty.
        var fa = new FunctionArgument().WithIntList(productMasterIds).WithString(BestmixDomainType.ProductMaster.Name);
        var result = await ExecuteFunction(ApiFunction.GetActiveProductIdsToAddToComposition, new Product(), fa);
        return result.Result.Json.FromJson<List<int>>();
    }

    /// <summary>
    /// Adds the row's icon to the code cell when the row has an image; otherwise the decoration
    /// stays empty.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var decorator = new NorrorelGridCellDecoration();
        var row = compositionRow.CurrentRow;
        if (row.Image != null)
        {
            decorator.Icons.Add(new NorrorelGridIcon(row.Image));
        }
        return decorator;
    }
    
    /// <summary>
    /// Same as the code decorator, but uses the replacement material's image for the replace-with
    /// code cell.
    /// </summary>
    private NorrorelGridCellDecoration CompositionReplaceWithCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var decorator = new NorrorelGridCellDecoration();
        var row = compositionRow.CurrentRow;
        if (row.ReplaceWithImage != null)
        {
            decorator.Icons.Add(new NorrorelGridIcon(row.ReplaceWithImage));
        }
        return decorator;
    }

    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        // An empty selection returns before the confirmation dialog is shown.
        if (!selection.Any())
        {
            return;
        }

        // Only a Yes answer removes anything; the dialog result is assumed non-null.
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing, BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question)!.Value)
        {
            // Remove selected materials from "to-search for-materialTypedIds"
            RemoveFromMaterialTypedIds(selection);

            // Remove selected materials from listview
            _sharedState.CompositionRows.RemoveRange(selection);

            // The grid selection is cleared because it would still point at rows that were just
            // removed.
            CompositionContext!.SelectedItems.Clear();

            _sharedState.HasPendingChanges = HasPendingChanges = true;

            // De actie "vervangen aangifte" kan eventueel niet meer gebruikt worden
            NotifyOfPropertyChange(() => IsReplaceDeclarationActionEnabled);
        }
    }

    /// <summary>
    /// Active product rows are tracked under their product master's typed id, so that key is removed
    /// rather than the product's own typed id.
    /// </summary>
    private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
    {
        foreach (var compositionRow in selection)
        {
            // Non-product rows, and product rows not used as an active product, are tracked under
            // their own typed id.
            if (compositionRow.MaterialType != BestmixDomainType.Product || !compositionRow.MaterialAsActiveProduct)
            {
                // Remove materials which are not a product immediately
                _sharedState.MaterialTypedIds.Remove(compositionRow.MaterialTypedId);
            }
            else
            {
                // Only Products can have duplicates for product masters, 
                // therefore having multiple products for the same product master makes it extra work to determine the removal of 
                // the product master material when retrieving the record afterwards
                _sharedState.MaterialTypedIds.Remove(NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, ((ListProduct) compositionRow.Material).ProductMasterId));
            }
        }
    }
    
    /// <summary>
    /// The copy-to-new-version checkbox is added only when recipe versions are on; the action
    /// lookup is always added.
    /// </summary>
    public void CreateMainCustomFieldViewContext()
    {
        var viewBuilder = new NorrorelFormContext<SelectRecipeCompositionMaterialsToReplaceViewModel>();
        if (_appSettings.UseRecipeVersions)
        {
            viewBuilder
                .AddFieldCheckBox(BestmixToken.UILabel_CopyRecipesToBeReplacedToNewVersion, x => x.ReplaceToNewVersion, ReplaceToNewVersionChanged);
        }
        viewBuilder
            .AddFieldEnumLookup(BestmixToken.UiLabel_Action, x => x.ActionName, () => ActionList, ActionChanged, DisplayWidth.X600);
        viewBuilder.Entity = this;
        viewBuilder.ShowLabels = true;
        MainCustomFieldViewContext = viewBuilder;
    }

    public void CreateAdditionalCustomFieldViewContext()
    {
        var viewBuilder = new NorrorelFormContext<SelectRecipeCompositionMaterialsToReplaceViewModel>();
        // The declaration checkbox exists only with the UseDeclaration feature. Its enabled state
        // is re-read from IsReplaceDeclarationActionEnabled, which SelectedReplaceBy and
        // RemoveMaterials notify.
        if (Permissions.HasFeature(BestmixFeature.UseDeclaration, false))
        {
            viewBuilder
                .AddFieldCheckBox(BestmixToken.UILabel_KeepRecipeDeclarationSettings, x => x.ReplaceDeclaration, ReplaceDeclarationChanged)
                .WithDynamicIsEnabled(() => IsReplaceDeclarationActionEnabled)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.BatchProcessing, BestmixToken.MsgBox_KeepRecipeDeclarationSettingsInformationTitle, BestmixToken.MsgBox_KeepRecipeDeclarationSettingsInformationMessage, this));
        }
        viewBuilder.Entity = this;
        viewBuilder.ShowLabels = true;
        AdditionalCustomFieldViewContext = viewBuilder;
    }

    /// <summary>
    /// Like the declaration handler, this keeps the view model property, the shared state and the
    /// stored user setting in step, then marks changes pending.
    /// </summary>
    private Task ReplaceToNewVersionChanged(bool replaceToNewVersion)
    {
        ReplaceToNewVersion = replaceToNewVersion;
        _sharedState.ReplaceToNewVersion = replaceToNewVersion;
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_BatchProcessingReplaceToNewVersion.Name, ReplaceToNewVersion.ToJson());
        _sharedState.HasPendingChanges = HasPendingChanges = true;
        return Task.CompletedTask;
    }
    
    private Task ActionChanged(string action)
    {
        ActionName = action;
        _sharedState.ActionName = action;
        // Composition cells become read-only unless the action is replace-on-top or
        // replace-as-part. The null-conditional call skips this when no rows are loaded.
        _sharedState.CompositionRows?.ForEach(x => x.IsReadOnlyComposition = !BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(action));
        _sharedState.HasPendingChanges = HasPendingChanges = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The stored setting is the value SelectedReplaceBy forces to false when the action becomes
    /// unavailable.
    /// </summary>
    private Task ReplaceDeclarationChanged(bool replaceDeclaration)
    {
        ReplaceDeclaration = replaceDeclaration;
        _sharedState.ReplaceDeclaration = replaceDeclaration;
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_BatchProcessingReplaceDeclaration.Name, ReplaceDeclaration.ToJson());
        _sharedState.HasPendingChanges = HasPendingChanges = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The amount fields are kept mutually exclusive per row. Setting one clears the others, except
    /// that a quantity and its unit are kept together.
    /// </summary>
    public async Task CompositionColumnChanged(string fieldName, List<RowCellValue> listRowCellArg)
    {
        foreach (var rowCellValue in listRowCellArg)
        {
            if (rowCellValue.CurrentRow is BatchProcessingChangeCompositionMaterialRow material)
            {
                var changeRecipeCompositionValue = material.CompositionValue;
                switch (fieldName)
                {
                    case "VisualAmountAbsolute":
                        // An absolute amount clears the percentage, the quantity and the unit.
                        // Example: entering 25 leaves only VisualAmountAbsolute = 25.
                        changeRecipeCompositionValue.VisualAmountAbsolute = (double?)rowCellValue.CellValue;
                        changeRecipeCompositionValue.VisualAmountPercentage = null;
                        changeRecipeCompositionValue.VisualQuantity = null;
                        changeRecipeCompositionValue.QuantityUnitId = null;
                        break;
                    case "VisualAmountPercentage":
                        changeRecipeCompositionValue.VisualAmountPercentage = (double?)rowCellValue.CellValue;
                        changeRecipeCompositionValue.VisualAmountAbsolute = null;
                        changeRecipeCompositionValue.VisualQuantity = null;
                        changeRecipeCompositionValue.QuantityUnitId = null;
                        break;
                    case "VisualQuantity":
                        // A quantity clears both amounts but keeps the unit, since the quantity is
                        // expressed in that unit.
                        changeRecipeCompositionValue.VisualQuantity = (double?)rowCellValue.CellValue;
                        changeRecipeCompositionValue.VisualAmountAbsolute = null;
                        changeRecipeCompositionValue.VisualAmountPercentage = null;
                        break;
                    case "QuantityUnitId":
                        // A unit clears both amounts but keeps any quantity already entered.
                        changeRecipeCompositionValue.QuantityUnitId = ((ListUnit) rowCellValue.CellValue)!.Id;
                        changeRecipeCompositionValue.VisualAmountAbsolute = null;
                        changeRecipeCompositionValue.VisualAmountPercentage = null;
                        break;
                }

                // Changes are marked pending for every row in the list, even when the field name
                // matches no case.
                _sharedState.HasPendingChanges = HasPendingChanges = true;
            }
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Wraps one unit cell into a list so it goes through the same per-row rules.
    /// </summary>
    public async Task QuantityUnitColumnChanged(RowCellValue rowCellArg)
    {
        await CompositionColumnChanged("QuantityUnitId", [rowCellArg]);
    }

    /// <summary>
    /// Only marks changes as pending; the edited constraint values are not copied anywhere here.
    /// </summary>
    private async Task MaterialConstraintChanged(string fieldName, List<RowCellValue> listRowCellArg)
    {
        _sharedState.HasPendingChanges = HasPendingChanges = true;
        await Task.CompletedTask;
    }
}

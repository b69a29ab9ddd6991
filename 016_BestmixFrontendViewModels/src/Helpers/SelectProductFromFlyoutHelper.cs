/*
 * Resolves a chosen product master to one concrete product version. A master already in the
 * caller's list is rejected with a warning. Otherwise the versions linked to it are fetched from
 * the server as JSON and optionally narrowed to allowed ids. A single remaining version is
 * returned directly; several are offered in a selection dialog, newest version first. Null comes
 * back when the master is rejected, no version remains or the dialog is not confirmed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class SelectProductFromFlyoutHelper
{
    public static async Task<ListProduct?> OnChooseProductMasterProductVersionSelected(ViewModelBase owner, IEnumerable<IHasId> entities, List<int> existingProductMasterIds, HashSet<int>? productIdsOnly = null)
    {
        // Only the first entity is used; an empty sequence makes First throw before any check
        // runs.
        var productMasterId = entities.First().Id;

        // Ist der MasterProduct bereits in der Liste? => Meldung
        if (existingProductMasterIds.Any(x => x == productMasterId))
        {
            owner.DialogProvider.ShowMessageBox(owner,
                                                       BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct,
                                                       BestmixToken.Field_ProductVersion,
                                                       MsgBoxButton.OK,
                                                       MsgBoxImage.Warning);
            return null;
        }

        // Hole alle ProductVersion anhand der ProductMasterId
        var productVersionsJson = (await owner.ExecuteFunction(
            ApiFunction.GetProductsLinkedToMaster,
            new Product(),
            new FunctionArgument().WithInt(productMasterId))).Result.Json;
        // The deserialized list is treated as non-null from here on.
        var productVersions = productVersionsJson.FromJson<List<ListProduct>>()!;

        // Wenn nur ProduktIds zugelassen sind (z.B. bei Preislistenberechnung) => filtern
        if (productIdsOnly.IsNotNullOrEmpty())
        {
            // Filtering happens only for a non-empty set, so null or empty means no restriction.
            // Example: versions 10, 11, 12 with the set {11} leave only 11, which the
            // single-version branch then returns without a dialog.
            productVersions = productVersions.Where(p => productIdsOnly.Contains(p.Id)).ToList();
        }

        // Keine ProductVersion => Meldung
        if (productVersions.IsNullOrEmpty())
        {
            owner.DialogProvider.ShowMessageBox(owner, NorrorelTranslateToken.MsgBox_NoProductsForMaster, NorrorelTranslateToken.MsgBox_NoProductsForMasterTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
            return null;
        }

        // One version needs no user choice.
        if (productVersions.Count == 1)
        {
            return productVersions.First();
        }

        // Mehrere ProductVersions => Dialog anzeigen
        productVersions = productVersions.OrderByDescending(x => x.Version).ToList();
        // The dialog lists exactly the sorted versions passed as the override.
        var dlg = new SelectProductFromListControlDialogViewModel(false, null, itemsOverride: productVersions);

        if (await owner.DialogProvider.ShowDialog(dlg, owner))
        {
            // Only a confirmed dialog yields a selection; cancelling falls through to null.
            return dlg.SelectedItem;
        }

        return null;
    }
}

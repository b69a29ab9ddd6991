/*
 * Deletes approval roles after the user confirms. It first asks the server which products are
 * linked to the selected roles. If any are linked, it shows a dedicated warning and, on yes, has
 * the server remove those role statuses and update the products. Otherwise it shows the plain
 * multi-delete prompt. After a yes in either branch, roles are deleted one at a time with progress
 * text, and each is removed from the pending dictionary once deleted.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(DeleteConfirmationViewModel))]
public class DeleteApprovalRoleConfirmationViewModel : DeleteConfirmationViewModel
{
    public DeleteApprovalRoleConfirmationViewModel(ITabManager tabManager, IEnumerable<ListApprovalRole> entities)
        : base(BestmixDomainType.ApprovalRole, tabManager, entities)
    {
    }

    public override async Task DeleteAll()
    {
        // Only entries whose CanBeDeleted is true are kept; a null value counts as false.
        var entities = EntitiesToDeleteDict.Values.Where(x => x.CanBeDeleted.GetValueOrDefault()).Select(x => x.Entity).ToList();
        // Sends the role ids as an int list and deserializes the JSON result. That same list is
        // sent back later for cleanup.
        var statusesAffected = (await ApiClient.ExecuteFunction(ApiFunction.GetProductsWithApprovalRoleLinks, new ApprovalRole(), new FunctionArgument().WithIntList(entities.Select(x => x.Id)))).Result.Json.FromJson<List<ProductApprovalRoleStatus>>();

        if (statusesAffected.Any())
        {
            // A null dialog result is treated as no.
            DeleteConfirmed = DialogProvider.ShowMessageBox(this,
                NorrorelTranslateToken.MsgBox_DeleteMultiConfirmationApprovalRoles.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                buttons:MsgBoxButton.YesNo, image:MsgBoxImage.None) ?? false;

            if (DeleteConfirmed)
            {
                // The status cleanup finishes before any role is deleted. Answering no here leaves
                // both products and roles untouched.
                await ApiClient.ExecuteFunction(ApiFunction.DeleteRoleStatusesAndUpdateProducts, new ApprovalRole(), new FunctionArgument().WithJsonObject(statusesAffected));
            }
        }
        else
        {
            DeleteConfirmed = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_DeleteMultiConfirmation.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                buttons: MsgBoxButton.YesNo, image: MsgBoxImage.None) ?? false;
        }

        // Both branches set DeleteConfirmed, so this single check covers either path.
        if (DeleteConfirmed)
        {
            IsProcessing = true;
            ShowProgressBar = true;

            // The busy indicator is disposed when the block exits, including when an exception is
            // thrown.
            using (new BusyIndicator(this, EntitiesContext, ReferencesContext))
            {
                int counter = 0;
                int totalcount = entities.Count();

                foreach (IListObject entity in entities.ToList())
                {
                    // Progress and elapsed time are reset for each entity.
                    ProgressPercentage = 0;
                    ElapsedTime = string.Empty;
                    // With three roles, the second one shows counter 1 and remaining 2.
                    NorrorelTranslateToken token = NorrorelTranslateToken.DeleteProgress.WithParams(entity.DisplayValue, counter, totalcount - counter);
                    EntitiesContext.BusyStatus.DisplayToken = token;
                    ReferencesContext.BusyStatus.DisplayToken = token;
                    await DeleteSingle(entity);
                    // The entry is removed only after its delete completes. If a delete throws,
                    // that entry and any later ones stay in the dictionary.
                    EntitiesToDeleteDict.Remove(entity.Id);
                    counter++;
                }
            }

            IsProcessing = false;
            ShowProgressBar = false;
            ElapsedTime = string.Empty;
        }
    }
}

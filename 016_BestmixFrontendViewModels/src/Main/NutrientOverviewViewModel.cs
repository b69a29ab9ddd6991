/*
 * Extends the nutrient list overview with two ribbon actions and with notification handling that
 * keeps the displayed units current. Changing a nutrient's type follows a fixed order: exactly one
 * row must be selected, and a dialog picks the new type. Then an edit view model is created,
 * initialized and opened, and a where-referenced search may veto the change. Only after that is
 * the server function run and the entity shown in a tab. Unit system switches reload the whole
 * list, while created or updated nutrients get their unit ids recomputed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Management.Nutrients;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFrom(typeof(OverviewViewModel<ListNutrient>))]
public class NutrientOverviewViewModel : BestmixOverviewViewModel<ListNutrient>
{
    #region protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()

    /// <inheritdoc />
    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var buttons = await base.CreateGroupedButtons();

        // Batch processing is visible only with both the feature and the function permission; its
        // can-execute is always true, so visibility is the only gate.
        buttons.AddToSpecificGroup(30,
            new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing,
                CommandBuilder.Create(BatchProcessing), () => true, 100).WithIsVisible(Permissions.HasFeature(BestmixFeature.BatchProcessing, false)
                                                                            && Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientFunction_BatchProcessing,  false)));

        // The type change button is shown by function permission but can run only while the user
        // has update access.
        buttons.AddToSpecificGroup(25,
            new NorrorelMenuButton(BestmixToken.Button_ChangeNutrientType, NorrorelImage.Replace,
                CommandBuilder.CreateAsync(ChangeNurientType), () => HasAccessUpdate, 95).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientFunction_ChangeType, false)));

        return buttons;
    }

    #endregion

#region public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)

    /// <inheritdoc />
    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        await base.HandleAsync(key, cancellationToken);

        // Other keys are handled by the base class alone; a unit system switch forces a full
        // reload because the displayed units depend on it.
        if (key == BestmixWorkingDatasetKey.UnitSystemId)
        {
            await RefreshData(true);
        }
    }

#endregion

    #region private void BatchProcessing()

    private void BatchProcessing()
    {
        var vm = new SelectBatchProcessingViewModel<ListNutrient>(GetSelectedItemsWithUpdatePermission(), this);
        DialogProvider.ShowDialog(vm);
    }

    #endregion

    #region private async Task ChangeNurientType()

    private async Task ChangeNurientType()
    {
        List<ListNutrient> selectedNutrients = GetSelectedListObjects();
        // Zero or several selected rows are rejected with an information message. For example,
        // selecting two nutrients shows the message and changes nothing.
        if (selectedNutrients.Count != 1)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_ChangeTooManyNutrientType,
                BestmixToken.UiLabel_ChangeNutrientType,
                MsgBoxButton.Ok,
                MsgBoxImage.Information);
            return;
        }

        ListNutrient selectedNutrinet = selectedNutrients.FirstOrDefault();
        var vm = new ChangeNutrientTypeViewModel(selectedNutrinet);
        // The type is changed only when the dialog returns true; cancelling leaves the nutrient
        // untouched.
        if (await ApplicationServices.DialogProvider.ShowDialog(vm))
        {
            await ChangeType(selectedNutrinet, vm.NutrintType);
        }
    }

    #endregion

    #region private async Task ChangeType(ListNutrient selectedNutrient, BestmixNutrientType selectedType)

    private async Task ChangeType(ListNutrient selectedNutrient, BestmixNutrientType selectedType)
    {
        var vm = await CreateEditViewModel(selectedNutrient);

        // If the created view model is not a NutrientEditViewModel, the method ends without any
        // change.
        if (vm is NutrientEditViewModel nutvm)
        {
            // Initialization must come before OpenEntity, and the entity must be open before
            // CheckForUsage reads nutvm.Entity.
            await nutvm.OnInitialized();
            await nutvm.OpenEntity(selectedNutrient.Id);

            if (!await CheckForUsage(nutvm.Entity, selectedType))
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_ChangeNutrientTypeBlockingRelation,
                    BestmixToken.UiLabel_ChangeNutrientType,
                    MsgBoxButton.Ok,
                    MsgBoxImage.Information);
                // A vetoed change closes the entity again, because the tab is opened only on
                // success.
                await nutvm.CloseEntity();
                return;
            }

            // The new type is sent as its name in a string argument. After that the after-open
            // hook runs and the edit view is shown in a tab.
            await ExecuteFunction(ApiFunction.ChangeNutrientType, nutvm.Entity, new FunctionArgument().WithString(selectedType.Name));
            await nutvm.OnAfterEntityOpened();

            await TabManager.OpenTab(nutvm, nutvm.DomainType);
        }
    }

    #endregion

    /// <summary>
    /// Returns false when the change must be blocked. Only quantitative nutrients are checked; any
    /// other nutrient returns true without a server call.
    /// </summary>
    private async Task<bool> CheckForUsage(Nutrient entity, BestmixNutrientType selectedType)
    {
        if (entity.IsQuantitative)
        {
            // Asks the server which objects reference this nutrient and deserializes the JSON
            // result into RefMap entries.
            var query = await ExecuteFunction(NorrorelApiFunction.SearchWhereReferenced, entity, new FunctionArgument().WithInt(entity.Id));
            var refMaps = query.Result.Json.FromJson<List<RefMap>>();

            foreach (var refMap in refMaps)
            {
                // The first matching reference ends the search: a product master reference with
                // this exact blob value, or any enzyme model reference, blocks the change.
                if (refMap.SourceDomainType == BestmixDomainType.ProductMaster.RefMapId && refMap.SourceBlob == 57)
                {
                    return false;
                }

                if (refMap.SourceDomainType == BestmixDomainType.EnzymeModel.RefMapId)
                {
                    return false;
                }
            }
        }

        return true;
    }

    #region public override async Task HandleAsync(List<EntityNotification> notifications, CancellationToken cancellationToken)

    /// <inheritdoc />
    public override async Task HandleAsync(List<EntityNotification> notifications, CancellationToken cancellationToken)
    {
        // Unit system changes count only when made by this client, whereas the nutrient changes
        // below are taken from all notifications.
        List<EntityNotification> selfNotifications = notifications.Where(x => x.IsSelfOriginated).ToList();

        var unitSystemNotifications = selfNotifications.Where(x => x.DomainObjectType == BestmixDomainType.UnitSystem.Name).ToList();
        if (unitSystemNotifications.Any())
        {
            var wds = new WorkingDataSet(ClientContext);
            // A reload happens only if one of the changed unit systems is the one currently active
            // in the working dataset.
            if (unitSystemNotifications.Any(x => wds.UnitSystemId == x.EntityId))
            {
                await RefreshData(true);
            }
        }

        var nutrientNotifications = notifications
            .Where(x => x.DomainObjectType == BestmixDomainType.Nutrient.Name)
            .Where(x => x.Action == EntityAction.Create || x.Action == EntityAction.Update).ToList();
        if (nutrientNotifications.Any() )
        {
            // Liste neu laden, damit die Einheit bei Änderung am Eintrag oder dem Einheitensystem
            // aktualisiert wird
            var cws = new WorkingDataSet(ClientContext);
            var us = cws.UnitSystem;
            // Base units are set on the active unit system first, so the formatters below return
            // ids that follow the application settings.
            us.SetBaseUnits(new ApplicationSettings(ClientContext));

            IEnumerable<int> nutrientNotificationsIds = nutrientNotifications.Select(x => x.EntityId);
            // Cached list entries for the notified ids are updated in place, each getting the
            // three unit ids from its own formatter.
            foreach (ListNutrient listNutr in ApiClient.ListObjectCache.Get<ListNutrient>(nutrientNotificationsIds))
            {
                var formatter = us.GetFormatter(listNutr.Id);

                listNutr.WeightBaseUnitId = formatter.WeightBaseUnitId;
                listNutr.VolumeBaseUnitId = formatter.VolumeBaseUnitId;
                listNutr.AbsoluteUnitId = formatter.AbsoluteUnitId;
            }
        }

        // The base class receives every notification, so changes made by other clients show too.
        await base.HandleAsync(notifications, cancellationToken);
    }

    #endregion
}

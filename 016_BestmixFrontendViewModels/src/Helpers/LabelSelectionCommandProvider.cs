/*
 * Provides the commands behind label-definition rows that let the user choose extra languages or
 * servings in a selection dialog, or clear them. Each select command casts the untyped row to the
 * interface or row type it needs and opens the dialog through a shared helper. It then writes the
 * returned id collection back to the row. The helpers run the dialog on the current thread's
 * dispatcher. If the user confirms, they return ids in the order set in the dialog. If the user
 * cancels, they rebuild the collection from the entities already saved, so the row is reassigned
 * with its previous selection. The clear commands complete synchronously and replace the row's
 * collection with an empty one of the matching domain type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas.Servings;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class LabelSelectionCommandProvider
{
    /// <summary>
    /// pmRow must implement IHasExtraLanguages, or the cast throws InvalidCastException.
    /// </summary>
    public static async Task SelectExtraLanguages(ViewModelBase viewModel, object pmRow)
    {
        var row = ((IHasExtraLanguages)pmRow);
        var dataSource = row.ExtraLanguages;

        var collection = await GetEntitiesFromSelection<ListDataLanguage, EntityIdBlobCollection>(
            viewModel,
            dataSource,
            NorrorelImage.Language,
            BestmixToken.Field_ExtraLanguages,
            UserSettingKey.Recipe_Declaration_ExtraLanguagesGrid,
            BestmixToken.Button_RemoveLanguages);

        row.ExtraLanguageIds = collection;
    }

    public static async Task SelectServings(ViewModelBase viewModel, object pmRow)
    {
        var row = ((IHasServings)pmRow);
        var dataSource = row.Servings;

        // Servings use BlockingEntityIdBlobCollection and hide descriptions in the dialog, unlike
        // languages.
        var collection = await GetEntitiesFromSelection<ListServing, BlockingEntityIdBlobCollection>(
            viewModel,
            dataSource,
            BestmixImage.Serving,
            BestmixToken.Navigation_Servings,
            UserSettingKey.Recipe_Declaration_ServingsGrid,
            BestmixToken.Button_RemoveServings, showDescriptions: false);

        row.ServingIds = collection;
    }
    
    /// <summary>
    /// Besides the serving ids, this also writes back which serving carries the property label. The
    /// value becomes null when the confirmed dialog has none marked.
    /// </summary>
    public static async Task SelectServingsWithPropertyLabelId(ViewModelBase viewModel, object pmRow)
    {
        var row = ((ProductMasterLabelDefinitionRow)pmRow);

        var servingsInfo = await GetServingsFromSelection(
            viewModel,
            row.Servings,
            row.ServingPropertyLabelId,
            BestmixImage.Serving,
            BestmixToken.Navigation_Servings,
            UserSettingKey.Recipe_Declaration_ServingsGrid,
            BestmixToken.Button_RemoveServings);

        (var collection, int? servingPropertyLabelId) = servingsInfo;
        
        row.ServingIds = collection;
        row.ServingPropertyLabelId = servingPropertyLabelId;
    }

    public static Task ClearExtraLanguages(object pmRow)
    {
        var row = ((IHasExtraLanguages)pmRow);
        row.ExtraLanguageIds = new EntityIdBlobCollection(BestmixDomainType.DataLanguage, []);

        return Task.CompletedTask;
    }

    public static Task ClearServings(object pmRow)
    {
        var row = ((IHasServings)pmRow);
        // The collection is built with only its domain type, leaving its ids empty, unlike the
        // language clear which passes an empty list explicitly.
        row.ServingIds = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The new() constraint lets one method build either collection type. DomainTypeName is looked
    /// up from the domain type registered for TListObject, and the null-forgiving operator means an
    /// unregistered type would surface as a NullReferenceException.
    /// </summary>
    private static Task<TBlobCollection> GetEntitiesFromSelection<TListObject, TBlobCollection>(
        ViewModelBase viewModel,
        System.Collections.Generic.List<TListObject> savedEntities,
        NorrorelImage image,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey gridUserSettingKey,
        NorrorelTranslateToken removeEntitiesToken,
        bool showDescriptions = true)
        where TListObject : class, IListObjectWithCodeDesc
        where TBlobCollection : EntityIdBlobCollection, new()
    {
        // InvokeAsync with an async lambda yields an operation wrapping a Task of the result.
        // Task.Unwrap turns this into a Task that completes only when the dialog has closed and
        // the collection is built.
        return Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
        {
            var dlg = new SelectEntitiesDialogViewModel<TListObject, EntityWithSequence>(
                image,
                displayToken,
                gridUserSettingKey,
                removeEntitiesToken,
                savedEntities,
                showDescriptions);

            bool ok = await viewModel.DialogProvider.ShowDialog(dlg, viewModel);

            if (ok)
            {
                // Ids follow the dialog's Sequence values, not selection order. For example, ids
                // 10, 20 and 30 with sequences 2, 1 and 3 give [20, 10, 30].
                var ids = dlg.SequencedEntities.OrderBy(x => x.Sequence).Select(x => x.Entity.Id);
                return new TBlobCollection
                {
                    DomainTypeName = NorrorelDomainType.GetByType(typeof(TListObject))!.Name,
                    EntityIds = new NorrorelObservableCollection<int>(ids),
                };
            }

            // Cancelling returns the saved entities' ids in their existing list order, so the
            // caller can assign the result unconditionally.
            return new TBlobCollection
            {
                DomainTypeName = NorrorelDomainType.GetByType(typeof(TListObject))!.Name,
                EntityIds = new NorrorelObservableCollection<int>(savedEntities.Select(x => x.Id))
            };
        }).Task.Unwrap();
    }
    
    private static Task<(BlockingEntityIdBlobCollection, int?)> GetServingsFromSelection(
        ViewModelBase viewModel,
        System.Collections.Generic.List<ListServing> savedEntities,
        int? servingPropertyLabelId,
        NorrorelImage image,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey gridUserSettingKey,
        NorrorelTranslateToken removeEntitiesToken)
    {
        return Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
        {
            var dlg = new SelectServingsDialogViewModel(
                image,
                displayToken,
                gridUserSettingKey,
                removeEntitiesToken,
                savedEntities,
                servingPropertyLabelId);

            bool ok = await viewModel.DialogProvider.ShowDialog(dlg, viewModel);

            if (ok)
            {
                var ids = dlg.SequencedEntities.OrderBy(x => x.Sequence).Select(x => x.Entity.Id);


                // The first sequenced serving flagged as ServingPropertyLabel supplies the new
                // label id. If several are flagged, the one with the earliest position in
                // SequencedEntities wins.
                var newServingPropertyLabelId = dlg.SequencedEntities.FirstOrDefault(x => x.ServingPropertyLabel)?.Entity.Id;
                
                return (new BlockingEntityIdBlobCollection
                {
                    DomainTypeName = NorrorelDomainType.GetByType(typeof(ListServing))!.Name,
                    EntityIds = new NorrorelObservableCollection<int>(ids),
                }, newServingPropertyLabelId);
            }

            // On cancel the label id passed in is returned unchanged alongside the saved serving
            // ids.
            return (new BlockingEntityIdBlobCollection
            {
                DomainTypeName = NorrorelDomainType.GetByType(typeof(ListServing))!.Name,
                EntityIds = new NorrorelObservableCollection<int>(savedEntities.Select(x => x.Id))
            }, servingPropertyLabelId);
        }).Task.Unwrap();
    }
}
